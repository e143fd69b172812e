/*
 * Whether a transition plays in, out, or both.
 */
namespace Causality.Model.Data
{
    public enum TransitionType
    {
        In,
        Out,
        InAndOut
    }
}
