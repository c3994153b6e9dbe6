namespace ProFit.Application.MVC
{
    /// <summary>
    /// The two selection screens: choosing a hearing aid and its details.
    /// </summary>
    public enum SelectionViewType
    {
        HASelect,
        HADetails,

        // 042 Commands/Directors: names the commands and directors use (HearingAidSelection is HASelect; the rest take the next numbers)
        BookStyleSelection,
        InitialView,
        OrderPromptView,
        SelectAid,
        SelectRimConfiguration,
        HearingAidSelection = HASelect,

        // 105 SimulateProducts: the fitting option selection view (next number)
        FittingOption = 7,

        // members the application main part (042) uses
        SimulateProductDetails = 8,
        SimulateProducts = 9
    }
}
