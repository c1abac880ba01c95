using ezCapture.DataContext;
using System;
using System.Windows.Input;

namespace ezCapture.DrawItem
{
    /// <summary>
    /// 편집 도구의 마우스 처리. 편집창 캔버스의 마우스 이벤트가 DIMouse* 를 부르고(sender 는 캔버스),
    /// 도구를 바꿀 때 Cancel 이 불립니다. 끝난 항목은 HandleDrewingItem 으로 알립니다.
    /// </summary>
    public interface IDrawItemMouseFunction
    {
        void Cancel();

        event EventHandler<DrewItem> HandleDrewingItem;
        event EventHandler<UndoRedoActionContext> HandleModifyItem;

        void DIMouseDown(object sender, MouseButtonEventArgs e);
        void DIMouseMove(object sender, MouseEventArgs e);
        void DIMouseUp(object sender, MouseButtonEventArgs e);
    }
}
