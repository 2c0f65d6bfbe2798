namespace Talrelia.ViewPoint.Data
{
    public abstract class ViewPointObject
    {
        public enum DataSource { Live, Local }

        // Where the object's data came from: the live voting services or the simulator
        public DataSource Source { get; set; }
    }
}
