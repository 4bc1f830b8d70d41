namespace Challenger
{
    /// <summary>
    /// Unit of measure; DatabaseHelper.GetUm returns these names.
    /// </summary>
    public enum UmType
    {
        Km,
        Mi
    }
}
