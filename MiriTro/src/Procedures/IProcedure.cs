namespace MiriTro.Procedures
{
    /// <summary>
    /// Marks the procedure classes that ProcedureManager finds by their [Procedure] attribute.
    /// </summary>
    public interface IProcedure
    {
    }
}
