// Stand-in for the maker's framework converter Fenravik.Core.Wpf.JsonConverters.CoreSolidColorBrushJsonConverter:
// a SolidColorBrush is stored as its colour, "#AARRGGBB".
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace Fenravik.Core.Wpf.JsonConverters;

public class CoreSolidColorBrushJsonConverter : JsonConverter<SolidColorBrush>
{
    public override SolidColorBrush Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(reader.GetString()));
    }

    public override void Write(Utf8JsonWriter writer, SolidColorBrush value, JsonSerializerOptions options)
    {
        var color = value.Color;
        writer.WriteStringValue($"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}");
    }
}
