/*
 * A graph layout control for the Lync relationship graph whose layout runs only while CanLayout is
 * true; callers wrap bulk changes in BeginUpdate and EndUpdate.
 */
namespace Pellenex.ValvaRo.Search.Graph
{
    using GraphSharp.Controls;
    using System;
    using System.Windows;

    public class RelationshipGraphLayout : GraphLayout<LyncPerson, Relationship<LyncPerson>, LyncRelationshipGraph<LyncPerson>>
    {
        /// <summary>Indicates whether the graph can perform layout</summary>
        private bool canLayout;

        /// <summary>Gets a value indicating whether the graph can perform layout</summary>
        protected override bool CanLayout
        {
            // The field starts false, so no layout happens until EndUpdate has been called once.
            get { return this.canLayout; }
        }

        public void BeginUpdate()
        {
            this.canLayout = false;
        }

        public void EndUpdate()
        {
            this.canLayout = true;
        }

        protected override void OnLayoutFinished()
        {
            // An ArgumentOutOfRangeException from the base handler is caught and dropped, so it
            // does not leave this method.
            try
            {
                base.OnLayoutFinished();
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }
    }
}
