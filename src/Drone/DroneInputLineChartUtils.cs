/*
 * Draws three curves of the stick-response formula into an XCharts LineChart and redraws them
 * every 0.2 seconds for the life of the object. Each curve takes one entry of input_P_E_List: x is
 * the linear factor and y is the exponential factor. The curve is sampled at every integer in the
 * inputV2 range, and the shared exponential value is applied to all three. AddDataSeries builds a
 * styled smooth line series seeded with three fixed points.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using XCharts.Runtime;

namespace Drone
{
    public class DroneInputLineChartUtils : MonoBehaviour
    {
        public LineChart lineChart;
        /// <summary>
        /// Inclusive sample range. The default of -100 to 100 gives 201 points per curve.
        /// </summary>
        public Vector2Int inputV2 = new Vector2Int(-100, 100);
        public float exponential = 2f;
        public List<Vector2> input_P_E_List = new List<Vector2>()
        {
            new Vector2(9, 330), new Vector2(8, 330), new Vector2(7, 330)
        };

        IEnumerator Start()
        {
            while (true)
            {
                LineUpdateData();
                yield return new WaitForSeconds(0.2f);
            }
            

        }
        public void LineUpdateData()
        {
            // Assumes the chart already has at least three series and the list has at least three
            // entries; series i pairs with list entry i.
            for (int i = 0; i < 3; i++)
            {
    Debug.LogWarning(9998);

                lineChart.GetSerie(i).data.Clear();
                for (var j = inputV2.x; j <= inputV2.y; j++)
                {
                    lineChart.GetSerie(i).AddData(j, TransformInput(j, input_P_E_List[i].x, input_P_E_List[i].y));
                }
            }
        }
        private void AddDataSeries(string name, Color color)
        {
            var serie = lineChart.AddSerie<Line>(name);
            serie.showDataDimension = 2;
            serie.symbol.show = true;
            serie.lineStyle.width = 2;
            serie.lineType = LineType.Smooth;
            serie.itemStyle.color = color;
            serie.animation.enable = true;
            serie.AddData(22, 11);
            serie.AddData(33, 22);
            serie.AddData(44, 33);
        }
        // Update is called once per frame
        void Update()
        {

        }
        /// <summary>
        /// Sign times the absolute-value power keeps the curve odd-symmetric for any exponent.
        /// Example with p 9, e 330, exponent 2: input 2 gives 18 + 4 × 330 = 1338, and input -2
        /// gives -1338. Input 0 gives 0.
        /// </summary>
        public float TransformInput(float input, float p, float e)
        {
            return input * p + Mathf.Pow(Mathf.Abs(input), exponential) * Mathf.Sign(input) * e;
        }
    }
}
