/*
 * Enumerates five cropping choices: four fixed ratios named by width and height, plus free.
 */
namespace DocumentCapture
{
    internal enum CroppingAspect
    {
        Aspect4_3,
        Aspect3_2,
        Aspect16_9,
        Aspect1_1,
        AspectFree
    }
}
