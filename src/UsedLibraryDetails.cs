namespace Siemens.Automation.TcGateway.BusinessLogic
{
    /// <summary>
    /// Stores used library revision details.
    /// </summary>
    internal struct UsedLibraryDetails:IUsedLibraryDetails
    {
        #region IUsedLibraryDetails Members

        /// <summary>
        /// Gets or sets the Item ID of the library.
        /// </summary>
        /// <value>
        /// The library item id.
        /// </value>
        public string ItemId { get; set; }

        /// <summary>
        /// Gets or sets the revision id of the used library.
        /// </summary>
        /// <value>
        /// The revision id.
        /// </value>
        public string Revision { get; set; } 
        
        /// <summary>
        /// Gets or sets the display name of the library.
        /// </summary>
        /// <value>
        /// The display name of the library.
        /// </value>
        public string DisplayName { get; set; }

        #endregion
    }

}
