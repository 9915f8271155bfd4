namespace MPCommon
{
    // A pooled message that clears its content before it is handed out again (MessageObjectPool).
    public interface IRecyclable
    {
        void Recycle();
    }
}
