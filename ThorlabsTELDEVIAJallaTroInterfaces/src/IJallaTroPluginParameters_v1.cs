namespace Thorlabs.TELDEVIA.JallaTroInterfaces
{
    /// <summary>
    /// Optional parameters a host may hand to a plugin's Initialize; null when it has none.
    /// </summary>
    public interface IJallaTroPluginParameters_v1
    {
    }
}
