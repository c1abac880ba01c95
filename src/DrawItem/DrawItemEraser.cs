/*
 * Declares an internal class with only an empty constructor and no state.
 */
using ezCapture.DataContext;
using System.Windows;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace ezCapture.DrawItem
{
    internal class DrawItemEraser
    {
        public DrawItemEraser()
        {
        
        }

    }
}
