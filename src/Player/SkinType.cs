namespace Player
{
    public enum SkinType
    {
        Player,
        Commoner,
        Cook,
        Racoon
    }
}
