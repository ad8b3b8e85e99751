// Stands in for GraphSharp.Controls' GraphLayout: a canvas showing the bound graph, each vertex by its text on a
// circle and each edge as a line. Relayout queues the layout on the dispatcher when CanLayout allows, CancelLayout
// drops a queued one, OnLayoutFinished runs once it is drawn, and highlighted vertices and edges are drawn in red.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using QuikGraph;

namespace GraphSharp.Controls
{
    public class GraphLayout<TVertex, TEdge, TGraph> : Canvas
        where TVertex : class
        where TEdge : IEdge<TVertex>
        where TGraph : class, IBidirectionalGraph<TVertex, TEdge>
    {
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register("Graph", typeof(TGraph),
            typeof(GraphLayout<TVertex, TEdge, TGraph>), new PropertyMetadata(null, (d, e) => ((GraphLayout<TVertex, TEdge, TGraph>)d).Relayout()));

        private readonly Dictionary<TVertex, TextBlock> vertices = new Dictionary<TVertex, TextBlock>();
        private readonly Dictionary<TEdge, Line> edges = new Dictionary<TEdge, Line>();
        private readonly HashSet<object> highlighted = new HashSet<object>();
        private DispatcherOperation layout;

        public TGraph Graph
        {
            get { return (TGraph)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }

        protected virtual bool CanLayout
        {
            get { return true; }
        }

        public void Relayout()
        {
            if (CanLayout && Graph != null)
            {
                CancelLayout();
                layout = Dispatcher.BeginInvoke(new Action(Layout), DispatcherPriority.Background);
            }
        }

        public void CancelLayout()
        {
            if (layout != null && layout.Status == DispatcherOperationStatus.Pending)
            {
                layout.Abort();
            }
        }

        public void HighlightVertex(TVertex vertex, object highlightInfo)
        {
            highlighted.Add(vertex);
            Paint();
        }

        public void RemoveHighlightFromVertex(TVertex vertex)
        {
            highlighted.Remove(vertex);
            Paint();
        }

        public void HighlightEdge(TEdge edge, object highlightInfo)
        {
            highlighted.Add(edge);
            Paint();
        }

        public void RemoveHighlightFromEdge(TEdge edge)
        {
            highlighted.Remove(edge);
            Paint();
        }

        protected virtual void OnLayoutFinished()
        {
            Paint();
        }

        private void Layout()
        {
            Children.Clear();
            vertices.Clear();
            edges.Clear();
            var all = Graph.Vertices.ToList();
            var radius = Math.Max(100.0, all.Count * 30 / Math.PI);
            var places = new Dictionary<TVertex, Point>();
            for (var i = 0; i < all.Count; i++)
            {
                var angle = 2 * Math.PI * i / all.Count;
                places[all[i]] = new Point(radius * (1 + Math.Cos(angle)), radius * (1 + Math.Sin(angle)));
            }

            foreach (var edge in Graph.Edges)
            {
                var line = new Line { X1 = places[edge.Source].X, Y1 = places[edge.Source].Y, X2 = places[edge.Target].X, Y2 = places[edge.Target].Y, StrokeThickness = 1 };
                edges[edge] = line;
                Children.Add(line);
            }

            foreach (var vertex in all)
            {
                var text = new TextBlock { Text = vertex.ToString(), Background = Brushes.White };
                SetLeft(text, places[vertex].X);
                SetTop(text, places[vertex].Y);
                vertices[vertex] = text;
                Children.Add(text);
            }

            Width = Height = 2 * radius + 100;
            OnLayoutFinished();
        }

        private void Paint()
        {
            foreach (var pair in vertices)
            {
                pair.Value.Foreground = highlighted.Contains(pair.Key) ? Brushes.Red : Brushes.Black;
            }

            foreach (var pair in edges)
            {
                pair.Value.Stroke = highlighted.Contains(pair.Key) ? Brushes.Red : Brushes.Gray;
            }
        }
    }
}
