public enum HoverableAnimType
{
    None,
    Scale
}
