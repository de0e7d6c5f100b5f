namespace WrapForCS
{
    /// <summary>
    /// Declares no members; it can be instantiated, but it exposes no operations.
    /// </summary>
    public class UtilWrap
    {
    }
}
