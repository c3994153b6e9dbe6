/*
 * Codes model tags 0 to 18: sixteen test tags at 0 to 15, then speech enhancement, null steering
 * and speech presence probability, so SpeechEnhancement is 16 here but 0 as a model id.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DnnModelTagDefaultSet
    {
        Test1 = 0,
        Test2 = 1,
        Test3 = 2,
        Test4 = 3,
        Test5 = 4,
        Test6 = 5,
        Test7 = 6,
        Test8 = 7,
        Test9 = 8,
        Test10 = 9,
        Test11 = 10,
        Test12 = 11,
        Test13 = 12,
        Test14 = 13,
        Test15 = 14,
        Test16 = 15,
        SpeechEnhancement = 16,
        NullSteering = 17,
        SpeechPresenceProbability = 18,
    }
}
