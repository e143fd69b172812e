/*
 * Names the available visual themes, with Default listed first.
 */
namespace Causality.Model.Data
{
    public enum ThemeName
    {
        Default,
        LilyPond,
        Lava,
        Crystals,
        SkyGarden,
        Home
    }
}
