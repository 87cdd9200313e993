/*
 * Stores a latitude and longitude pair as doubles, created empty or from both values, and Clone
 * returns the result of TypeUtil.DeepCopy applied to the instance.
 */
using BraneNix.Lib.Core.Util;
using System;

namespace BraneNix.Lib.Core
{
    [Serializable]
    public class Position
    {

        #region メンバ変数
        /// <summary>
        /// 緯度
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// 経度
        /// </summary>
        public double Lng { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Position()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Position(double Lat, double Lng)
        {
            // The parameters share the property names, so this. is required; without it each value
            // would be assigned to itself and both coordinates would stay 0.
            this.Lat = Lat;
            this.Lng = Lng;
        }

        /// <summary>
        /// 自身の値を返す
        /// </summary>
        /// <returns></returns>
        public Position Clone()
        {
            return TypeUtil.DeepCopy(this);
        }

        #endregion
    }
}
