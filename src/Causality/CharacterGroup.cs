/*
 * Names the four character groups, identified by colour.
 */
namespace Causality
{
    public enum CharacterGroup
    {
        Purple,
        Blue,
        Green,
        Orange
    }
}
