// Stand-in for psecrlibrary's request classes: each encodes its kind of transaction and its values as tags.
namespace psecrlibrary
{
    public abstract class BaseRequestCs
    {
        public const ushort TagType = 0x9001, TagAmount = 0x9002, TagCashback = 0x9003, TagCurrency = 0x9004,
            TagTimestamp = 0x9005, TagCrn = 0x9006, TagFlag = 0x9007, TagCode = 0x9008, TagExtraData = 0x9009;

        private readonly TLVContainerCs container = new TLVContainerCs();

        protected BaseRequestCs(byte type)
        {
            put(TagType, type);
        }

        protected void put(ushort tag, long value)
        {
            byte[] bytes = TLVSerealizatorCs.fromNumber(value);
            container.add(tag, ref bytes);
        }

        protected void put(ushort tag, byte[] value)
        {
            container.add(tag, ref value);
        }

        public TLVContainerCs encode()
        {
            return container;
        }
    }

    /// <summary>Requests carrying an amount, a timestamp and a currency.</summary>
    public abstract class AmountRequestCs : BaseRequestCs
    {
        protected AmountRequestCs(byte type, long amount, long timestamp, uint currency) : base(type)
        {
            put(TagAmount, amount);
            put(TagTimestamp, timestamp);
            put(TagCurrency, currency);
        }
    }

    /// <summary>Requests carrying only a timestamp.</summary>
    public abstract class TimedRequestCs : BaseRequestCs
    {
        protected TimedRequestCs(byte type, long timestamp) : base(type)
        {
            put(TagTimestamp, timestamp);
        }
    }

    public class SaleRequestCs : AmountRequestCs { public SaleRequestCs(long amount, long timestamp, uint currency) : base(1, amount, timestamp, currency) { } }
    public class RefundRequestCs : AmountRequestCs { public RefundRequestCs(long amount, long timestamp, uint currency) : base(4, amount, timestamp, currency) { } }
    public class PreauthRequestCs : AmountRequestCs { public PreauthRequestCs(long amount, long timestamp, uint currency) : base(7, amount, timestamp, currency) { } }
    public class CompletionRequestCs : AmountRequestCs { public CompletionRequestCs(long amount, long timestamp, uint currency) : base(8, amount, timestamp, currency) { } }
    public class PreauthVoidRequestCs : AmountRequestCs { public PreauthVoidRequestCs(long amount, long timestamp, uint currency) : base(9, amount, timestamp, currency) { } }

    public class SaleCashRequestCs : AmountRequestCs
    {
        public SaleCashRequestCs(long amount, long cashback, long timestamp, uint currency) : base(2, amount, timestamp, currency)
        {
            put(TagCashback, cashback);
        }
    }

    public class BillPaymentRequestCs : AmountRequestCs
    {
        public BillPaymentRequestCs(long amount, long timestamp, uint currency, ref byte[] extraData) : base(6, amount, timestamp, currency)
        {
            put(TagExtraData, extraData);
        }
    }

    /// <summary>Void of the transaction with reference crn; the amount is sent only when given.</summary>
    public class VoidRequestCs : BaseRequestCs
    {
        public VoidRequestCs(long crn, int flag, string code) : base(3)
        {
            put(TagCrn, crn);
            put(TagFlag, flag);
            if (code != null) put(TagCode, System.Text.Encoding.UTF8.GetBytes(code));
        }

        public VoidRequestCs(long crn, int flag, string code, long amount) : this(crn, flag, code)
        {
            put(TagAmount, amount);
        }
    }

    public class SettleRequestCs : BaseRequestCs
    {
        public SettleRequestCs(long amount) : base(10)
        {
            put(TagAmount, amount);
        }
    }

    public class BalanceRequestCs : TimedRequestCs { public BalanceRequestCs(long timestamp) : base(5, timestamp) { } }
    public class GetRecordRequestCs : TimedRequestCs { public GetRecordRequestCs(long timestamp) : base(13, timestamp) { } }
    public class LogonRequestCs : TimedRequestCs { public LogonRequestCs(long timestamp) : base(14, timestamp) { } }
    public class CardVerificationRequestCs : TimedRequestCs { public CardVerificationRequestCs(long timestamp) : base(16, timestamp) { } }
    public class TestRequestCs : TimedRequestCs { public TestRequestCs(long timestamp) : base(17, timestamp) { } }
    public class PingRequestCs : TimedRequestCs { public PingRequestCs(long timestamp) : base(18, timestamp) { } }
}
