/*
 * Builds a random humanoid monster name by filling a bracketed word pattern through Template.
 */
namespace Engine
{
    internal class Generator
    {
        public Generator()
        {
        }

        public static string NewHumanoidMonster()
        {
            return Template.Pattern("[noun] [creature] of [noun] [place]");
        }
    }
}
