using System.ComponentModel;


namespace ProFit.Application.GlobalViews.Navigation
{
    public enum WorkflowId
    {
        /// <summary>
        /// Undefined sits outside the ascending range of real workflows.
        /// </summary>
        Undefined = -1,

        //The indices are left in ascending order to help designers
        [Description("Preparation")]
        Preparation = 0,
        [Description("Fitting")]
        Fitting = 1,
        [Description("Follow-Up")]
        Followup = 2
    }
}
