namespace AppPos.Models
{
    /// <summary>
    /// Operation type numbers (ID_Type): 3 is the point-of-sale sale.
    /// </summary>
    public enum transactionstype
    {
        Achat = 3
    }
}
