namespace ReminderCore
{
    /// <summary>Told by the core when the user's language changes.</summary>
    public interface IListenerCulture
    {
        void ChangedCulture();
    }

    public interface IListenerMessager
    {
    }

    public interface IListenerConnector
    {
    }
}
