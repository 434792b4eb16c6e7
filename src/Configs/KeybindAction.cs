namespace Configs
{
    public enum KeybindAction
    {
        SkinRadial,
        AnimationRadial,
        Scan,
        Copy
    }
}
