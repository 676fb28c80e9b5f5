/*
 * Defines five named enum values, numbered one through five.
 */
namespace JaldaTia
{
    public enum Tags
    {
        /// <summary>
        /// Starting at 1 leaves the default value 0 unnamed; later members count up, so tag5 is 5.
        /// </summary>
        tag1 = 1,
        tag2,
        tag3,
        tag4,
        tag5,
    }
}
