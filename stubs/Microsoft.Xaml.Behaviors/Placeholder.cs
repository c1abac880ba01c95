namespace Microsoft.Xaml.Behaviors { }
