namespace CobraMote.Infrastructure
{
    /// <summary>
    /// The program's service locator. It reads the resolver it was given on every call, so types
    /// registered after Initialize resolve as well.
    /// </summary>
    public static class IoC
    {
        private static SimpleDependencyResolver mResolver;

        public static void Initialize(SimpleDependencyResolver resolver)
        {
            mResolver = resolver;
        }

        public static T Resolve<T>()
        {
            return mResolver.Resolve<T>();
        }
    }
}
