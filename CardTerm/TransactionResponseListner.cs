/*
 * Collects a transaction result from psecrlibrary callbacks into one Odgovor and exposes flags for
 * a caller to poll. onComplete copies TLV tags into Receipt, Message, Payment, Status, ErrNumber,
 * Amount and Crn, each in its own try, then sets txnDone; onInternalError stores the error and
 * sets txnDone too. onTimerUpdate marks a pending request with its timeout, which
 * resetRequestReceived clears. resetListner clears all flags but keeps the last Odgovor.
 */
using System;
using System.Text;

namespace CardTerm;

internal class TransactionResponseListner : psecrlibrary.ResponseCallbackCs
{
    private Odgovor _rezultat;
    private bool requestReceived = false;
    private int extendToSec = 0;

    private bool txnDone = false;

    public TransactionResponseListner()
    {
        _rezultat = new Odgovor();
    }

    /// <summary>
    /// Order matters: a failed read puts its exception text in Message and a field name in
    /// ErrNumber, but later steps can overwrite them. A failed Receipt read is replaced by tag
    /// 40967's Message, and a failed Status by tag 40972's ErrNumber.
    /// </summary>
    public override void onComplete(psecrlibrary.TLVContainerCs response)
    {
        try
        {
            _rezultat.Receipt = Encoding.UTF8.GetString(response.get(40968));
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "Receipt";
        }
        try
        {
            _rezultat.Message = Encoding.UTF8.GetString(response.get(40967));
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "Message";
        }
        try
        {
            _rezultat.Payment = GetPayment(response);
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "Payment";
        }
        try
        {
            // Numeric tags are turned into hex text and parsed in base 16, so bytes 01 2C give
            // "012C" and then 300.
            _rezultat.Status = Convert.ToInt32(tagDataToStr(response, 40964),16);
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "ErrNumber";
        }
        try
        {
            _rezultat.ErrNumber = Encoding.UTF8.GetString(response.get(40972));
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "ErrNumber";
        }
        try
        {
            _rezultat.Amount = Convert.ToInt32(tagDataToStr(response, 40962), 16);
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "Amount";
        }
        try
        {
            // Crn is parsed as a 64-bit hex value and stored as decimal text, so 00 00 30 39 gives
            // "12345".
            _rezultat.Crn = Convert.ToInt64(tagDataToStr(response, 40961), 16).ToString();
        }
        catch (Exception e)
        {
            _rezultat.Message = e.Message;
            _rezultat.ErrNumber = "Crn";
        }
        txnDone = true;
    }

    public override void onInternalError(int resultType, string message)
    {
        _rezultat.Message = message;
        _rezultat.ErrNumber = resultType.ToString();
        txnDone = true;
    }

    /// <summary>
    /// Each timer update marks a request as pending and keeps the latest timeout, which getExtendTo
    /// returns.
    /// </summary>
    public override void onTimerUpdate(int timeout)
    {
        requestReceived = true;
        extendToSec = timeout;
    }


    /// <summary>
    /// Check if request from PED got from PS green button
  /// </summary>
    public bool isRequest()
    {
        return requestReceived;
    }
    public bool isTxnDone()
    {
        return txnDone;
    }
    /// <summary>
    /// reset listener after green button pressed
  /// </summary>
    public void resetRequestReceived()
    {
        if (requestReceived)
        {
            requestReceived = false;
        }
    }

    public int getExtendTo()
    {
        return extendToSec;
    }

    /// <summary>
    /// reset listener for new transaction
  /// </summary>
    public void resetListner()
    {
        // _rezultat is not reset, so any field the next transaction does not set keeps its
        // previous value.
        requestReceived = false;
        extendToSec = 0;
        txnDone = false;
    }

    public Odgovor GetOdgovor()
    {
      return _rezultat;
    }

    /// <summary>
    /// A missing tag yields an empty string rather than null, leaving the numeric parse to the
    /// caller's try.
    /// </summary>
    private static string tagDataToStr(psecrlibrary.TLVContainerCs container, ushort tag)
    {
        byte[] b = container.get(tag);
        if (b != null)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }
        return "";
    }
    
    /// <summary>
    /// Tag 40973 is returned as lowercase hex with no separators, so bytes 0A FF give "0aff"; a
    /// missing tag gives an empty string.
    /// </summary>
    private static String GetPayment(psecrlibrary.TLVContainerCs container)
    {
      byte[] b = container.get(40973);
      if (b != null)
      {
        StringBuilder hex = new StringBuilder(100 + b.Length * 5);
        foreach (byte bt in b)
          hex.AppendFormat("{0:x2}", bt);
        return hex.ToString();
      }
      return "";
    }
}
