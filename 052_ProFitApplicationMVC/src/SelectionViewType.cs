namespace ProFit.Application.MVC
{
    /// <summary>
    /// The two selection screens: choosing a hearing aid and its details.
    /// </summary>
    public enum SelectionViewType
    {
        HASelect,
        HADetails,

        // 042 Commands/Directors, 105 SimulateProducts: names the commands, directors and the view factory use for the
        //  two selection views (another version's names): the product browser and the product details
        BookStyleSelection = HASelect,
        InitialView = HASelect,
        OrderPromptView = HADetails,
        SelectAid = HASelect,
        SelectRimConfiguration = HADetails,
        HearingAidSelection = HASelect,
        FittingOption = HADetails,
        SimulateProductDetails = HADetails,
        SimulateProducts = HASelect
    }
}
