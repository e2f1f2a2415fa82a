namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Data for one fiber from multi-fiber measurement.
    /// </summary>
    public class MPOFiber
    {
        /// <summary>
        /// Gets or sets whether the data for this fiber should be considered in assessing pass/fail.
        /// </summary>
        /// <value>true if the data should be considered; otherwise, false.</value>
        public bool ConsiderPF { get; set; }

        /// <summary>
        /// Gets or sets whether the data for this fiber passed its limits.
        /// </summary>
        /// <value>true if the data passed its limits; otherwise, false.</value>
        public bool Result { get; set; }

        /// <summary>
        /// Gets or sets power level measured.
        /// </summary>
        /// <value>Power in dBm.</value>
        public double Power { get; set; }

        /// <summary>
        /// Gets or sets the loss.
        /// </summary>
        /// <value>The loss.</value>
        public double Loss { get; set; }

        /// <summary>
        /// Gets or sets the margin (difference between loss and loss limit).
        /// </summary>
        /// <value>Positive or negative number.</value>
        public double Margin { get; set; }

        /// <summary>
        /// Gets or sets the reference value.
        /// </summary>
        /// <value>The reference value.</value>
        public double Reference { get; set; }
    }
}
