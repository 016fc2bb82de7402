namespace Tormera.Common.Data
{
    /// <summary>
    /// Checks stored data and mends what it finds wrong.
    /// </summary>
    public interface IVerifyAndRepair
    {
        void VerifyAndRepair();
    }
}
