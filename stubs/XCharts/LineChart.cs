// Stand-in for XCharts: a line chart holding its series and their data points (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace XCharts.Runtime
{
    public enum LineType { Normal, Smooth, StepStart, StepMiddle, StepEnd }

    public class SerieData
    {
        /// <summary>The point's values by dimension: x then y.</summary>
        public List<double> data = new List<double>();
    }

    public class SymbolStyle { public bool show = true; }

    public class LineStyle { public float width; }

    public class ItemStyle { public Color color; }

    public class AnimationStyle { public bool enable = true; }

    public class Serie
    {
        public string serieName;
        public int showDataDimension;
        public LineType lineType;
        public SymbolStyle symbol = new SymbolStyle();
        public LineStyle lineStyle = new LineStyle();
        public ItemStyle itemStyle = new ItemStyle();
        public AnimationStyle animation = new AnimationStyle();
        public List<SerieData> data = new List<SerieData>();

        /// <summary>
        /// Stores only the two values; XCharts also gives each SerieData its index within the
        /// serie.
        /// </summary>
        public SerieData AddData(double x, double y)
        {
            var point = new SerieData();
            point.data.Add(x);
            point.data.Add(y);
            data.Add(point);
            return point;
        }
    }

    public class Line : Serie { }

    public class BaseChart : MonoBehaviour
    {
        private readonly List<Serie> _series = new List<Serie>();

        public T AddSerie<T>(string serieName = null) where T : Serie, new()
        {
            var serie = new T { serieName = serieName };
            _series.Add(serie);
            return serie;
        }

        /// <summary>The serie at that index, or null.</summary>
        public Serie GetSerie(int serieIndex) => serieIndex >= 0 && serieIndex < _series.Count ? _series[serieIndex] : null;
    }

    public class LineChart : BaseChart { }
}
