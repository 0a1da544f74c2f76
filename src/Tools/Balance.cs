namespace SimServerApp.Tools
{
    /// <summary>
    /// Result holder: OperationSuccess stays false unless some code sets it, so CurrentBalance
    /// should not be read when it is false.
    /// </summary>
    public class Balance
    {
        public double CurrentBalance;
        public bool OperationSuccess = false;
    }
}
