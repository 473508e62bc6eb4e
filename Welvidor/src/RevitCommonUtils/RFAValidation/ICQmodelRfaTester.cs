namespace Welvidor.RevitCommonUtils.RFAValidation
{
    /// <summary>
    /// What the native model conversion hands its test text to (CQmodelRfaTester collects it).
    /// </summary>
    public interface ICQmodelRfaTester
    {
        void viewTestData(string data);
    }
}
