namespace Mellero.Common.Resource
{
    /// <summary>
    /// One animation of a character of the older format: a picture holding animationFrame
    /// columns and one row per direction.
    /// </summary>
    public class Character2DAnimSet : ResourceItem
    {
        public enum DirectionType
        {
            DIRTYPE_1,
            DIRTYPE_4,
            DIRTYPE_8,
        }

        /// <summary>
        /// How a character is shown. A sprite is a sliced 2D picture, so SPRITE and
        /// DISPLAY_SLICE2D are the same value.
        /// </summary>
        public enum DisplayType
        {
            MODEL,
            PARTICLE,
            SPRITE,
            DISPLAY_SLICE2D = SPRITE,
        }

        public DirectionType directionType = DirectionType.DIRTYPE_4;
        public int animationFrame = 1;
        public int animationSpeed = 1;
        public SliceAnimationSet.Item.AnimationType animationType = SliceAnimationSet.Item.AnimationType.ANIMTYPE_LOOP;
    }
}
