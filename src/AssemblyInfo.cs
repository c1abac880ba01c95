using System.Windows;

// 테마별 리소스는 없고, 사용자 지정 컨트롤의 기본 스타일은 이 어셈블리의 Themes/Generic.xaml 에 있다.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
