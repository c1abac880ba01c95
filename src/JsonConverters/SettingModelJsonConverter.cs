using ezCapture.DataContext;
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ezCapture.JsonConverters
{
    /// <summary>
    /// 설정 파일을 속성 하나씩 읽어, 이전 버전 파일이나 읽을 수 없는 값이 있어도 나머지를 불러옵니다.
    /// 없거나 읽지 못한 속성은 SettingModel 의 기본값을 유지합니다.
    /// </summary>
    public class SettingModelJsonConverter : JsonConverter<SettingModel>
    {
        public override SettingModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var model = new SettingModel();
            using JsonDocument document = JsonDocument.ParseValue(ref reader);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return model;
            }

            JsonSerializerOptions innerOptions = WithoutThisConverter(options);
            foreach (PropertyInfo property in typeof(SettingModel).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(JsonIgnoreAttribute)))
                {
                    continue;
                }

                // 저장된 이름은 [JsonPropertyName] 을 따른다 (예: Language → "SelectedLanguage").
                string name = property.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? property.Name;
                if (!document.RootElement.TryGetProperty(name, out JsonElement element) || element.ValueKind == JsonValueKind.Null)
                {
                    continue;
                }

                try
                {
                    // 속성에 붙은 [JsonConverter] (예: SolidColorBrush) 로 읽는다.
                    JsonConverterAttribute converterAttribute = property.GetCustomAttribute<JsonConverterAttribute>();
                    JsonSerializerOptions propertyOptions = converterAttribute == null
                        ? innerOptions
                        : WithoutThisConverter(options, converterAttribute.CreateConverter(property.PropertyType)
                            ?? (JsonConverter)Activator.CreateInstance(converterAttribute.ConverterType));
                    property.SetValue(model, element.Deserialize(property.PropertyType, propertyOptions));
                }
                catch (Exception)
                {
                    // 읽을 수 없는 값은 기본값으로 둔다.
                }
            }
            return model;
        }

        public override void Write(Utf8JsonWriter writer, SettingModel value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, WithoutThisConverter(options));
        }

        /// <summary>
        /// 이 변환기를 뺀 (그리고 extra 를 앞에 더한) 옵션 사본. 다시 이 변환기로 들어오지 않게 한다.
        /// </summary>
        private static JsonSerializerOptions WithoutThisConverter(JsonSerializerOptions options, JsonConverter extra = null)
        {
            var copy = new JsonSerializerOptions(options);
            for (int i = copy.Converters.Count - 1; i >= 0; i--)
            {
                if (copy.Converters[i] is SettingModelJsonConverter)
                {
                    copy.Converters.RemoveAt(i);
                }
            }
            if (extra != null)
            {
                copy.Converters.Insert(0, extra);
            }
            return copy;
        }
    }
}
