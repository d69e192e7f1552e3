/*
 * Four COM-visible SEPA direct debit sequence codes with values 1 to 4.
 */
namespace ZaldeVel.SepaObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum SepaDirectDebitSequenceType
    {
        FRST = 1,
        RCUR,
        FNAL,
        OOFF
    }
}
