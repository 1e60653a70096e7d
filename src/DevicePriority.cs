/*
 * Pairs a numeric device priority value with its display name.
 */
namespace MSI_util
{
    internal sealed class DevicePriority
    {
        public int Value { get; set; }
        public string Name { get; set; }
    }
}
