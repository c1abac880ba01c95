/*
 * Declares an internal class holding only an empty parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ezCapture.DrawItem
{
    class DrawItemSelector
    {
        public DrawItemSelector()
        {

        }
    }
}
