using System.Collections.Specialized;
using System.ComponentModel;
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Snap'n'Send's markup document and its undo history, as the editor drives them: one history per open
    /// markup, its objects and annotations bound (so their changes are recorded), restyles grouped into one step.
    /// </summary>
    public class SnapnSendTests
    {
        private static readonly PropertyChangedEventHandler Bound = (sender, e) => { };
        private static readonly NotifyCollectionChangedEventHandler Shown = (sender, e) => { };

        private static Markup OpenSession()
        {
            var markup = new Markup();
            UndoRedoManager.InitializeSession(markup);
            UndoRedoManager.SetCurrent(markup);
            markup.SSFObjects.CollectionChanged += Shown;
            return markup;
        }

        private static T AddBound<T>(Markup markup, T annotation) where T : SSFObject
        {
            markup.SSFObjects.Add(annotation);
            annotation.PropertyChanged += Bound;
            return annotation;
        }

        [Fact]
        public void RestyleOfTheSelection_UndoesAndRedoesAsOneStep()
        {
            Markup markup = OpenSession();
            try
            {
                var rectangle = AddBound(markup, new RectangleAnnotation());
                var polyLine = AddBound(markup, new PolyLineAnnotation());
                Color rectangleColor = rectangle.LineColor, polyLineColor = polyLine.LineColor;
                var blue = new Color(255, 0, 0, 255);

                UndoRedoManager.BeginUndoGroup();
                rectangle.LineColor = blue;
                polyLine.LineColor = blue;
                UndoRedoManager.EndUndoGroup();
                Assert.Equal(3, UndoRedoManager.UndoCount);

                UndoRedoManager.Undo();
                Assert.Same(rectangleColor, rectangle.LineColor);
                Assert.Same(polyLineColor, polyLine.LineColor);
                Assert.Equal(2, markup.SSFObjects.Count);

                UndoRedoManager.Redo();
                Assert.Same(blue, rectangle.LineColor);
                Assert.Same(blue, polyLine.LineColor);
                Assert.False(UndoRedoManager.CanRedo);
            }
            finally
            {
                UndoRedoManager.TerminateSession(markup);
            }
        }

        [Fact]
        public void UndoOfAnAddedAnnotation_TakesItOut_AndANewEditDropsTheRedo()
        {
            Markup markup = OpenSession();
            try
            {
                var first = AddBound(markup, new RectangleAnnotation());
                var second = AddBound(markup, new EllipseAnnotation());

                UndoRedoManager.Undo();
                Assert.Equal(new SSFObject[] { first }, markup.SSFObjects);
                Assert.True(UndoRedoManager.CanRedo);

                first.LineColor = new Color(255, 1, 2, 3);
                Assert.False(UndoRedoManager.CanRedo);
                UndoRedoManager.Redo();
                Assert.DoesNotContain(second, markup.SSFObjects);
            }
            finally
            {
                UndoRedoManager.TerminateSession(markup);
            }
        }

        [Fact]
        public void ChangesWhileLocked_LeaveNoHistory_AndEachMarkupKeepsItsOwn()
        {
            Markup edited = OpenSession();
            Markup other = new Markup();
            try
            {
                var rectangle = AddBound(edited, new RectangleAnnotation());
                UndoRedoManager.LockUndoRedo();
                rectangle.LineColor = new Color(255, 9, 9, 9);
                edited.SSFObjects.Add(new RectangleAnnotation());
                UndoRedoManager.UnLockUndoRedo();
                Assert.Equal(1, UndoRedoManager.UndoCount);

                UndoRedoManager.InitializeSession(other);
                UndoRedoManager.SetCurrent(other);
                // Filled before anything shows it: no undo step takes that content out again.
                other.SSFObjects.Add(new RectangleAnnotation());
                other.SSFObjects.CollectionChanged += Shown;
                other.SSFObjects.Add(new RectangleAnnotation());
                UndoRedoManager.Undo();
                Assert.Single(other.SSFObjects);
                Assert.False(UndoRedoManager.CanUndo);
                Assert.Equal(2, edited.SSFObjects.Count);

                UndoRedoManager.SetCurrent(edited);
                Assert.Equal(1, UndoRedoManager.UndoCount);
            }
            finally
            {
                UndoRedoManager.TerminateSession(edited);
                UndoRedoManager.TerminateSession(other);
            }
        }

        [Fact]
        public void AnEmptyGroup_IsNoUndoStep()
        {
            Markup markup = OpenSession();
            try
            {
                AddBound(markup, new RectangleAnnotation());
                UndoRedoManager.BeginUndoGroup();
                UndoRedoManager.EndUndoGroup();
                Assert.Equal(1, UndoRedoManager.UndoCount);
            }
            finally
            {
                UndoRedoManager.TerminateSession(markup);
            }
        }
    }
}
