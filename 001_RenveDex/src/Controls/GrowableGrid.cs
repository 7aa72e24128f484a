/*
 * Sizes a UniformGrid into a near-square layout for a changing number of members. The column count
 * comes from the member count and whether the area is wider than tall, and the rows follow from
 * it. The layout is recalculated when MemberCount changes, using the grid's own size, and whenever
 * the Container element is swapped or resized, using that element's size. Each MemberCount change
 * is also logged and broadcast as a MemberCountChangedEvent through the application's event
 * manager.
 */
using RenveDex.Events;
using RenveDex.Managers;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenveDex.Controls
{
    public class GrowableGrid : UniformGrid
    {
        public static readonly DependencyProperty ColumnMaxCountProperty = DependencyProperty.Register("ColumnMaxCount", typeof(int), typeof(GrowableGrid), new PropertyMetadata(4));
        public int ColumnMaxCount
        {
            get { return (int)GetValue(ColumnMaxCountProperty); }
            set { SetValue(ColumnMaxCountProperty, value); }
        }

        /// <summary>
        /// Default is 1; the callback runs only on real changes, so a repeated value sends no
        /// event.
        /// </summary>
        public static readonly DependencyProperty MemberCountProperty = DependencyProperty.Register(nameof(MemberCount), typeof(int), typeof(GrowableGrid),
    new PropertyMetadata(1, (o, e) => ((GrowableGrid)o).MemberCountChanged((int)e.OldValue, (int)e.NewValue)));

        public int MemberCount
        {
            get { return (int)GetValue(MemberCountProperty); }
            set { SetValue(MemberCountProperty, value); }
        }



        private void MemberCountChanged(int oldValue, int newValue)
        {
            // ActualWidth and ActualHeight are 0 before the first layout pass, and 0 by 0 is not
            // wider than tall, so the portrait table applies then.
            ResetGridLayout(newValue, ActualWidth, ActualHeight);
            LogManager.Instance.LogInfo($"GrowableGrid({GetHashCode()}): Sending MemberCountChanged event", false);
            RenveDex.Managers.EventManager.Instance.Send<MemberCountChangedEvent>(new MemberCountChangedEvent
            {
                OldValue = oldValue,
                NewValue = newValue
            });
        }

        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register("Container", typeof(FrameworkElement), typeof(GrowableGrid),
            new PropertyMetadata(ContainerChanged));

        public FrameworkElement Container
        {
            get { return GetValue(ContainerProperty) as FrameworkElement; }
            set { SetValue(ContainerProperty, value); }
        }

        private static void ContainerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var oldFrameworkElement = e.OldValue as FrameworkElement;
            var newFrameworkElement = e.NewValue as FrameworkElement;

            var growableGrid = sender as GrowableGrid;
            if (growableGrid == null)
            {
                return;
            }

            // The new container is subscribed and measured before the old one is released. A
            // container not yet laid out reports 0 by 0 and gets the portrait layout until its
            // first SizeChanged.
            if (newFrameworkElement != null)
            {
                growableGrid.SubscribeToAreaChanges(newFrameworkElement);
                growableGrid.ResetGridLayout(growableGrid.MemberCount, newFrameworkElement.ActualWidth, newFrameworkElement.ActualHeight);
            }

            if (oldFrameworkElement != null)
            {
                growableGrid.UnsubscribeFromAreaChanges(oldFrameworkElement);
            }
        }


        private void ContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size updatedSize = e.NewSize;
            // Each container resize reapplies the tables with the current MemberCount.
            ResetGridLayout(MemberCount, updatedSize.Width, updatedSize.Height);
        }


        private void SubscribeToAreaChanges(FrameworkElement container)
        {
            if (container == null)
            {
                return;
            }
            container.SizeChanged += ContainerSizeChanged;
        }

        private void UnsubscribeFromAreaChanges(FrameworkElement container)
        {
            if (container == null)
            {
                return;
            }
            container.SizeChanged -= ContainerSizeChanged;
        }

        private void ResetGridLayout(int memberCount, double updatedWidth, double updatedHeight)
        {
            int columnsCount = Columns;
            // Landscape table, for width strictly greater than height: up to 1 member gives 1
            // column, 2–4 give 2, 5–9 give 3 and 10–16 give 4. A square area takes the portrait
            // table.
            if (updatedWidth > updatedHeight)
            {
                if (memberCount < 2)
                {
                    columnsCount = 1;
                }
                else if (memberCount >= 2 && memberCount <= 4)
                {
                    columnsCount = 2;
                }
                else if (memberCount >= 5 && memberCount <= 9)
                {
                    columnsCount = 3;
                }
                else if (memberCount >= 10 && memberCount <= 16)
                {
                    columnsCount = 4;
                }
            }
            else
            {
                // Portrait table: up to 2 members give 1 column, 3–8 give 2, 9–15 give 3 and
                // exactly 16 gives 4. In either table, counts above 16 keep the current Columns.
                if (memberCount <= 2)
                {
                    columnsCount = 1;
                }
                else if (memberCount >= 3 && memberCount <= 8)
                {
                    columnsCount = 2;
                }
                else if (memberCount >= 9 && memberCount <= 15)
                {
                    columnsCount = 3;
                }
                else if (memberCount == 16)
                {
                    columnsCount = 4;
                }
            }

            // Reached when no table matched and Columns is still 0, the UniformGrid default;
            // returning avoids dividing by zero and leaves Rows and Columns as they are.
            if (columnsCount < 1)
            {
                return;
            }

            // Rows are members divided by columns, rounded up. In landscape, 7 members give 3
            // columns and 7 / 3 = 2 remainder 1, so 3 rows; in portrait, 7 give 2 columns and 4
            // rows. Zero members yield 0 rows, which UniformGrid treats as automatic.
            int minRows = Math.DivRem(memberCount, columnsCount, out int remaider);

            int rows = minRows + (remaider > 0 ? 1 : 0);
            Rows = rows;

            Columns = columnsCount;
        }
    }
}
