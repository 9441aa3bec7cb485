namespace BounceOS
{
    public static class CurrentOS
    {
        public enum Name { Windows, Mac, Linux }

#if BOUNCE_OS_MAC
        public const Name Is = Name.Mac;
#elif BOUNCE_OS_LINUX
        public const Name Is = Name.Linux;
#else
        public const Name Is = Name.Windows;
#endif
    }
}
