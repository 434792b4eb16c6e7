namespace Radial
{
    public enum RadialButtonType
    {
        Skin,
        Animation
    }
}
