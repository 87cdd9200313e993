/*
 * Map helpers that gather points and turn them into a padded bounding box. MergePoints flattens
 * loose positions and each area's four corners into one list, and CalcLimits reduces such a list
 * to four corner points enclosing it, alongside a fixed default position.
 */
using BraneNix.Lib.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BraneNix.Lib.Client
{
    public static class MapUtil
    {
        //北海道から福岡までをカバーする初期位置
        public static readonly Position DEFAULT_POSITION = new Position(35.3616275, 138.7290651);

        /// <summary>
        /// Null collections are skipped, so two nulls yield an empty list; loose positions come
        /// first, then each area's NE, NW, SE and SW corners in that order.
        /// </summary>
        public static IEnumerable<Position> MergePoints(ObservableCollection<Position> Positions, ObservableCollection<AreaInfo> Areas)
        {
            List<Position> result = new List<Position>();
            if (Positions != null)
            {
                result.AddRange(Positions);
            }
            if (Areas != null)
            {
                Areas.ToList().ForEach(area =>
                {
                    result.Add(area.NE);
                    result.Add(area.NW);
                    result.Add(area.SE);
                    result.Add(area.SW);
                });
            }
            return result;
        }


        /// <summary>
        /// Null input throws ArgumentNullException and an empty sequence throws ArgumentException,
        /// which guarantees that the extremes below are set before .Value is read.
        /// </summary>
        public static IEnumerable<Position> CalcLimits(IEnumerable<Position> Positions)
        {
            if (Positions == null)
            {
                throw new ArgumentNullException("Positions");
            }
            if (Positions.Any() == false)
            {
                throw new ArgumentException("Positions");
            }

            Double? minLat = null;
            Double? maxLat = null;
            Double? minLng = null;
            Double? maxLng = null;

            List<Position> result=new List<Position>();

            Positions.ToList().ForEach(pos =>
            {
                // The first point sets all four extremes because each starts without a value.
                if (minLat.HasValue == false || pos.Lat < minLat.Value)
                {
                    minLat = pos.Lat;
                }
                if (maxLat.HasValue == false || maxLat.Value < pos.Lat)
                {
                    maxLat = pos.Lat;
                }

                if (minLng.HasValue == false || pos.Lng < minLng.Value)
                {
                    minLng = pos.Lng;
                }
                if (maxLng.HasValue == false || maxLng.Value < pos.Lng)
                {
                    maxLng = pos.Lng;
                }

            });

            // Corners are pushed out by 0.001 on each side, ordered (maxLat,minLng),
            // (maxLat,maxLng), (minLat,minLng), (minLat,maxLng); points (35,139) and (36,140) give
            // (36.001,138.999), (36.001,140.001), (34.999,138.999), (34.999,140.001).
            result.Add(new Position(maxLat.Value+ 0.001, minLng.Value - 0.001));
            result.Add(new Position(maxLat.Value + 0.001, maxLng.Value + 0.001));
            result.Add(new Position(minLat.Value - 0.001, minLng.Value - 0.001));
            result.Add(new Position(minLat.Value - 0.001, maxLng.Value + 0.001));

            return result;
        }
    }
}
