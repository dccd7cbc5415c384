namespace Telbezo.Palplus.Integration.Controls.Base.Parameter
{
    /// <summary>
    /// The pages a tool parameter is shown on.
    /// </summary>
    public enum SmartSyringeGroupEnumeration
    {
        /// <summary>
        /// A parameter of the smart syringe: the details page.
        /// </summary>
        Mounted,

        /// <summary>
        /// A parameter of the tool only: the general page.
        /// </summary>
        NotMounted,

        /// <summary>
        /// A parameter of the smart syringe that the tool has too: both pages.
        /// </summary>
        MountedAndDateGeneral
    }
}
