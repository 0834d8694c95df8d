/*
 * Declares the COM-visible dual interface that callers use to start or cancel a terminal
 * transaction and receive OdgovorHandler events. It also declares the IComm contract that SendTCP
 * and SendUSB implement: send a framed request, send a cancel frame, and raise OnMessageCallback
 * for each reply.
 */
using System;
using System.Runtime.InteropServices;

namespace CardTerm
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComInterface
    {
        void Send2Pos(int typeTerm,int uuid,string ipadress, int port, string options, int komanda, long iznos, long dodiznos, uint valuta, string crid1, int speed, int print, string logfile, string title1, string title2, string title3,string title4);
        void Otkazi();
        event OdgovorHandler ReceiveMessage;
    }

    public interface IComm
    {
        void Send2Pos(byte[] request, string ipadress, int port, int speed, string Options, string LogFile);
        void CancelTransaction(byte[] request);
        event Action<Odgovor> OnMessageCallback;
    }

    [ComVisible(true)]
    public delegate void OdgovorHandler(Odgovor e);
}
