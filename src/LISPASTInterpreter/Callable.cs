namespace Belrabex.Utilities.LISPASTInterpreter
{
    /// <summary>
    /// A function value of the filter language: a global such as "any" or an evaluated lambda.
    /// </summary>
    public delegate object Callable(Context context, object[] parameters);
}
