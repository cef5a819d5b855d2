/*
 * Adds click-to-sort to a WPF ListView with GridView headers. After SetListView registers a
 * header-click handler, each click looks up a comparer by the header's text and sets it as the
 * view's CustomSort; clicking the same header again flips the direction. The sort arrow is moved
 * by removing the SortAdorner from the previously clicked header and adding a new one to the
 * clicked header. Both dictionaries need an entry for every clickable header's text before any
 * click arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Collections;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace WelbeVan
{
    public class CQListViewGridViewColumn
    {   
        /// <summary>
        /// Column Header Name <--> Means you need sort name
        /// </summary>
        public Dictionary<string, string> SortName { get; set; }
        /// <summary>
        /// Keyed by the same header text as SortName; each comparer's Direction is overwritten on
        /// every sort by that header.
        /// </summary>
        public Dictionary<string, SortComparer> SortCompare { get; set; }

        public CQListViewGridViewColumn()
        {   
            this.SortName = new Dictionary<string, string>();
            this.SortCompare = new Dictionary<string, SortComparer>();
        }

        ListView m_ListView = null;
        /// <summary>
        /// Adds a handler on each call, so calling this twice for one ListView handles every click
        /// twice.
        /// </summary>
        public void SetListView(ListView data)
        {
            m_ListView = data;
            m_ListView.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
        }

        /// <summary>
        /// A header missing from either dictionary throws KeyNotFoundException. The ItemsSource's
        /// default view must be a ListCollectionView, as it is for a List, or lcv is null and the
        /// CustomSort assignment throws. Direction is set before the comparer is assigned, so the
        /// re-sort already uses the new direction.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(m_ListView.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(SortName[sortBy], direction);
            ListCollectionView lcv = dataView as ListCollectionView;
            this.SortCompare[sortBy].Direction = direction;            
            lcv.CustomSort = this.SortCompare[sortBy];
        }        

        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;

        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // Padding is the filler header to the right of the last column, so clicks there do
            // nothing.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // A header that differs from the last one starts Ascending; a repeat click
                // alternates, e.g. Ascending, Descending, Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else if (_lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
                            
                // The header must be a string; any other header gives a null key, which the
                // dictionary lookups reject with an exception.
                string header = headerClicked.Column.Header as string;

                // Sorting comes before the arrow changes, so if it throws, the arrows and the
                // remembered header and direction stay as they were.
                Sort(header, direction);

                try
                {
                    if (_lastHeaderClicked != null)
                    {
                        AdornerLayer lastheaderlay = AdornerLayer.GetAdornerLayer(_lastHeaderClicked);

                        Adorner[] _lastadorns = lastheaderlay.GetAdorners(_lastHeaderClicked);
                        if (_lastadorns != null)
                        {
                            foreach (Adorner od in _lastadorns)
                            {
                                if (od is SortAdorner)
                                {
                                    lastheaderlay.Remove(od);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure while removing the old arrow is only traced, and the new arrow is
                    // still added below.
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }

                    {
                    CQGridViewColumnSortAdorner xx = new CQGridViewColumnSortAdorner();
                    AdornerLayer.GetAdornerLayer(headerClicked).Add(new SortAdorner(headerClicked, direction));
                    xx.SortDirection = direction;
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }
    }

    #region SortComparer
    /// <summary>
    /// Sort writes Direction and then uses the instance as the view's CustomSort, so Compare
    /// implementations read Direction to order ascending or descending.
    /// </summary>
    public abstract class SortComparer : IComparer
    {        
        public ListSortDirection Direction;
        public abstract int Compare(object x, object y);
    }
    #endregion
}
