using System;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// <para>An interface for objects that want common validation behavior defined and want to inform
    /// their existence to some other validation client if validation fails.</para>
    /// </summary>
    public interface IValidateInputs
    {
        /// <summary>
        /// <para>Executes the validation on this object.</para>
        /// </summary>
        /// 
        /// <remarks>
        /// <para>The object should <i>not</i> automatically execute validation when 
        /// properties are changed. The owner of the object should call the validation
        /// method explicitly when it wants it validated (for example, right before an
        /// operation is to be performed.</para>
        /// </remarks>
        /// 
        /// <returns>
        /// <para><c>true</c> if the inputs are valid, or <c>false</c> if any input validation fails.</para>
        /// </returns>
        bool ValidateInputs();

        /// <summary>
        /// <para>Occurs when the object's <see cref="IValidateInputs.ValidateInputs">ValidateInputs</see> method
        /// fails.</para>
        /// </summary>
        event EventHandler<ValidationFailedEventArgs> ValidationFailed;
    }
}
