namespace Sydenor.Backend.Device
{
    /// <summary>
    /// A sample source that can be stored as <see cref="SampleSourceData"/> and created again
    /// by <see cref="SampleSourceFactory.CreateSource"/>.
    /// </summary>
    public interface ISampleSourceSerializable : ISampleSource
    {
        SampleSourceData ToData();
    }

    /// <summary>
    /// A sample source stored as its own kind of <see cref="SampleSourceData"/>.
    /// </summary>
    public interface ISampleSourceSerializable<out T> : ISampleSourceSerializable where T : SampleSourceData
    {
        new T ToData();

        SampleSourceData ISampleSourceSerializable.ToData() => ToData();
    }
}
