namespace Animations
{
    public enum AnimationType
    {
        Idle,
        GuardSalute,
        Dance
    }
}
