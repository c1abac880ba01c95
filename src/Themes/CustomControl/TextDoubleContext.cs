/*
 * Holds a text value paired with a double.
 */
namespace ezCapture.Themes.CustomControl
{
    public class TextDoubleContext
    {
        public string Text { get; set; }
        public double Double { get; set; }
    }
}
