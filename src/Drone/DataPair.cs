/*
 * Serializable generic container holding two public values of independent types.
 */
using System;

namespace Drone
{
    [Serializable]
    public class DataPair<T1, T2>
    {
        public T1 Value1;
        public T2 Value2;
    }
}
