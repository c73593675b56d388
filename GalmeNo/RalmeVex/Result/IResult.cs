namespace GalmeNo.RalmeVex.Result
{
    /// <summary>
    /// Marks the outcome types of this namespace.
    /// </summary>
    public interface IResult
    {
    }
}
