/*
 * Lists the cells a straight line crosses between two cells by sampling points on the segment
 * joining their centres, in order from start to end, with no endpoints and no repeats.
 */
using System;
using System.Collections.Generic;

namespace TacticsFootball.Core
{
    public static class GridGeometry
    {
        public static List<GridCoord> LineCells(GridCoord from, GridCoord to)
        {
            var cells = new List<GridCoord>();
            var seen = new HashSet<GridCoord>();
            double x0 = from.X + 0.5;
            double y0 = from.Y + 0.5;
            double x1 = to.X + 0.5;
            double y1 = to.Y + 0.5;
            double distance = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
            // Three samples per unit of length: from (0,0) to (2,0) the samples land in columns 0,
            // 1, 1, 1 and 2, and only (1,0) is kept; adjacent or identical cells give an empty
            // list.
            int samples = Math.Max(1, (int)Math.Ceiling(distance * 3.0));
            for (int sample = 1; sample < samples; sample++)
            {
                double t = sample / (double)samples;
                int cellX = (int)Math.Floor(x0 + (x1 - x0) * t);
                int cellY = (int)Math.Floor(y0 + (y1 - y0) * t);
                var cell = new GridCoord(cellX, cellY);
                if (cell != from && cell != to && seen.Add(cell))
                {
                    cells.Add(cell);
                }
            }

            return cells;
        }
    }
}
