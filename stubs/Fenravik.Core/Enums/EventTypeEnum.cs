// Stand-in for the maker's framework enum Fenravik.Core.Enums.EventTypeEnum (the kind of event LogHelper records).
namespace Fenravik.Core.Enums;

public enum EventTypeEnum
{
    FolderOrService
}
