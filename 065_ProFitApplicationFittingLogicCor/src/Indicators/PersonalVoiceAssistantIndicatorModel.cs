/*
 * Composite indicator model for the personal voice assistant group; it adds no behaviour of its
 * own.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public class PersonalVoiceAssistantIndicatorModel : CompositeIndicatorModel
  {
    public PersonalVoiceAssistantIndicatorModel(IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes) : base(indicatorGroup, indicatorAttributes)
    {
    }
  }
}
