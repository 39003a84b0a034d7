// this structure is used to set each box to a color index instead of a string for performance improvements
public struct BoxColors
{
        public static int PURPLE = 0;
        public static int CYAN = 1;
        public static int ORANGE = 2;
        public static int RED = 3;
        public static int PINK = 4;
        public static int YELLOW = 5;
        /// <summary>
        /// FAILED is 6; PrefabsManager picks materials with colorId % 6, so it uses index 0.
        /// </summary>
        public static int FAILED = 6;
}
