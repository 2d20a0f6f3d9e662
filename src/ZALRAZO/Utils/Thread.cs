namespace ZALRAZO.Utils
{
    /// <summary>
    /// The name the command-line tools use for <see cref="Threading.Thread"/>.
    /// </summary>
    public class Thread : Threading.Thread { }
}
