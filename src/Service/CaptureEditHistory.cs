/*
 * Keeps the undo and redo history of edit actions in two stacks. A new action goes onto the undo
 * stack and empties the redo stack. Undo moves the top action from undo to redo, and Redo moves it
 * back; each returns the moved action for the caller to apply. For boundary line-color actions,
 * both moves swap the old and new brushes for fresh SolidColorBrush objects of the same colors
 * before returning the action.
 */
using ezCapture.Common;
using ezCapture.DataContext;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ezCapture.Service
{
    public class CaptureEditHistory
    {
        private Stack<UndoRedoActionContext> undoStack = new Stack<UndoRedoActionContext>();
        private Stack<UndoRedoActionContext> redoStack = new Stack<UndoRedoActionContext>();

        public bool CanUndo => undoStack.Count > 0;
        public bool CanRedo => redoStack.Count > 0;

        public void AddNewTask(UndoRedoActionContext data)
        {
            // Enumerating a Stack starts at the top, so only the most recent entry is compared. A
            // context pushed twice in a row is stored once, but an equal entry deeper in the stack
            // does not block the push.
            if (undoStack.FirstOrDefault() != data)
            {
                undoStack.Push(data);
            }
            // The redo stack is cleared even when the duplicate check skipped the push.
            redoStack.Clear(); // 새로운 작업이 추가되면 redo 스택을 비웁니다.
        }

        public UndoRedoActionContext Undo()
        {
            if (CanUndo)
            {
                UndoRedoActionContext lastState = undoStack.Peek();
                // Only the brush properties are replaced, here by rebuilding each brush from its
                // color string. The context object itself stays the same, and a null brush stays
                // null.
                if (lastState.ContentType == UndoRedoContentType.Boundary && lastState.BoundaryType == UndoRedoBoundaryType.LineColor)
                {
                    SolidColorBrush oldColor = null;
                    if (lastState.OldLineColor != null)
                    {
                        oldColor = UtilMng.Instance.ConvertStringToSolidColorBrush(lastState.OldLineColor.Color.ToString());
                    }
                    SolidColorBrush newColor = null;
                    if (lastState.NewLineColor != null)
                    {
                        newColor = UtilMng.Instance.ConvertStringToSolidColorBrush(lastState.NewLineColor.Color.ToString());
                    }
                    lastState.NewLineColor = newColor;
                    lastState.OldLineColor = oldColor;
                }
                // The peeked entry is pushed onto redo before Pop, so the returned object is the
                // same one now on top of the redo stack.
                redoStack.Push(lastState);
                return undoStack.Pop();
            }
            // Callers get null when there is nothing to undo and must check for it.
            return null;
        }

        public UndoRedoActionContext Redo()
        {
            if (CanRedo)
            {
                UndoRedoActionContext lastState = redoStack.Peek();
                // This mirrors the Undo branch, but it builds the new brushes directly from each
                // Color instead of going through a string.
                if (lastState.ContentType == UndoRedoContentType.Boundary && lastState.BoundaryType == UndoRedoBoundaryType.LineColor)
                {
                    SolidColorBrush oldColor = null;
                    if(lastState.OldLineColor != null)
                    {
                        oldColor = new SolidColorBrush(lastState.OldLineColor.Color);
                    }
                    SolidColorBrush newColor = null;
                    if (lastState.NewLineColor != null)
                    {
                        newColor = new SolidColorBrush(lastState.NewLineColor.Color);
                    }
                    
                    lastState.NewLineColor = newColor;
                    lastState.OldLineColor = oldColor;
                }
                undoStack.Push(lastState);
                return redoStack.Pop();
            }
            return null;
        }
    }
}
