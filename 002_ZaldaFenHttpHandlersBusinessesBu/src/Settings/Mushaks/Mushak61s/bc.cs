namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s;

/// <summary>A document of the register and the name of its kind.</summary>
sealed class bc<TTransaction, TType>(TTransaction transaction, TType transactionType)
{
    public TTransaction Transaction => transaction;
    public TType TransactionType => transactionType;
}
