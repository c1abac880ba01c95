// Stand-in for the maker's framework enum Fenravik.Core.Enums.EventNameEnum (the event LogHelper records).
namespace Fenravik.Core.Enums;

public enum EventNameEnum
{
    Do_Start,
    Do_Startup
}
