/*
 * Declares a generic delegate comparing two values of T as an int.
 */
namespace AlriNex.Support
{
    public delegate int Comparison<in T>(T x, T y);
}
