using System.Collections.Generic;

namespace VMS
{
    /// <summary>
    /// The live layouts as the wall (024 RallaFen) lays them out: a layout of N stores N device_live slots, the pages they fill (40,
    /// 60, 90, 160 and 240 are ten pages of 4, 6, 9, 16 and 24, one wall each), each page's grid, and which slot a cell
    /// of a page shows. Slots fill a page's cells row by row, but 13 and 8 have a large cell first, and 48 and 64 take
    /// the stored list in the order of 024's PermuteArray.
    /// </summary>
    public static class LiveLayout
    {
        private static readonly int[] PageSizes = { 1, 4, 6, 8, 9, 12, 13, 16, 20, 24, 25, 32, 36, 48, 64 };
        private static readonly int[] Columns = { 1, 2, 3, 4, 3, 4, 4, 4, 5, 6, 5, 8, 6, 8, 8 };
        private static readonly int[] Rows = { 1, 2, 2, 4, 3, 3, 4, 4, 4, 4, 5, 4, 6, 6, 8 };

        /// <summary>
        /// The cells of a page of one layout, each as x, y and span, in slot order.
        /// </summary>
        public static List<int[]> Cells(int layout)
        {
            int perPage = PerPage(layout);
            List<int[]> cells = new List<int[]>();
            if (perPage == 13)
            {
                cells.Add(new[] { 1, 1, 2 });
                for (int x = 0; x < 4; x++) cells.Add(new[] { x, 0, 1 });
                cells.AddRange(new[] { new[] { 0, 1, 1 }, new[] { 0, 2, 1 }, new[] { 3, 1, 1 }, new[] { 3, 2, 1 } });
            }
            else if (perPage == 8)
            {
                cells.Add(new[] { 0, 0, 3 });
                for (int y = 0; y < 3; y++) cells.Add(new[] { 3, y, 1 });
            }
            if (perPage == 13 || perPage == 8)
            {
                for (int x = 0; x < 4; x++) cells.Add(new[] { x, 3, 1 });
                return cells;
            }
            int columns, rows;
            Grid(layout, out columns, out rows);
            for (int i = 0; i < perPage; i++)
                cells.Add(new[] { i % columns, i / columns, 1 });
            return cells;
        }

        public static int PerPage(int layout)
        {
            return layout == 40 || layout == 60 || layout == 90 || layout == 160 || layout == 240 ? layout / 10 : layout;
        }

        public static int Pages(int layout)
        {
            return layout / PerPage(layout);
        }

        /// <summary>
        /// The columns and rows of a page's grid (a layout 024 has no grid for shows one cell).
        /// </summary>
        public static void Grid(int layout, out int columns, out int rows)
        {
            int i = System.Array.IndexOf(PageSizes, PerPage(layout));
            columns = i < 0 ? 1 : Columns[i];
            rows = i < 0 ? 1 : Rows[i];
        }

        /// <summary>
        /// The slot shown in cell x,y of a page, and the cell where that slot's pane starts (x, y of a large cell);
        /// -1 when no pane covers the cell.
        /// </summary>
        public static int SlotAt(int layout, int page, int x, int y, out int cellX, out int cellY)
        {
            List<int[]> cells = Cells(layout);
            for (int i = 0; i < cells.Count; i++)
            {
                int[] c = cells[i];
                if (x >= c[0] && x < c[0] + c[2] && y >= c[1] && y < c[1] + c[2])
                {
                    cellX = c[0];
                    cellY = c[1];
                    return (page - 1) * PerPage(layout) + Order(layout)[i];
                }
            }
            cellX = cellY = -1;
            return -1;
        }

        /// <summary>
        /// The page and cell that show a slot.
        /// </summary>
        public static int CellOf(int layout, int slot, out int x, out int y)
        {
            int perPage = PerPage(layout);
            int[] cell = Cells(layout)[System.Array.IndexOf(Order(layout), slot % perPage)];
            x = cell[0];
            y = cell[1];
            return slot / perPage + 1;
        }

        public static int PageOf(int layout, int slot)
        {
            return slot / PerPage(layout) + 1;
        }

        /// <summary>
        /// The stored slot that each cell of a page shows, in cell order: 024 reorders the list of 48 and 64 in runs of
        /// four into four buckets (PermuteArray).
        /// </summary>
        private static int[] Order(int layout)
        {
            int perPage = PerPage(layout);
            List<int>[] buckets = { new List<int>(), new List<int>(), new List<int>(), new List<int>() };
            for (int i = 0, col = 1; i < perPage; i++)
            {
                if (layout != 48 && layout != 64)
                    col = 0;
                else if (i % 4 == 0)
                    col += (i / 4) % 2 == 1 || i == layout / 2 ? 1 : -1;
                buckets[col].Add(i);
            }
            List<int> order = new List<int>();
            foreach (List<int> bucket in buckets) order.AddRange(bucket);
            return order.ToArray();
        }
    }
}
