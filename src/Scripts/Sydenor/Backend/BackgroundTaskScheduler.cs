namespace Sydenor.Backend
{
    /// <summary>
    /// Names the backend's background work. src/ only refers to this type (ContainerConfigurer's using alias);
    /// nothing calls a member of it, so it has none.
    /// </summary>
    public static class BackgroundTaskScheduler
    {
    }
}
