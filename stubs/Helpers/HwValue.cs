// Stand-in for the calibration library's helper functions: the value type of a hardware setting.
namespace Iris.cal_lib.helper_functions
{
    /// <summary>
    /// One hardware setting value.
    /// </summary>
    public struct HwValue<T>
    {
        public T val;

        public static implicit operator HwValue<T>(T value) => new HwValue<T> { val = value };
    }
}
