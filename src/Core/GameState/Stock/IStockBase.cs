/*
 * Contract for a stock item with numbered ports: it returns its Systems, lists attachments keyed
 * by port number, fetches one attachment by port and type, and attaches, detaches or clears an
 * item per port.
 */
using System.Collections.Generic;
using JALNERO.Core.Database;

namespace JALNERO.Core.GameState.Stock
{
    internal interface IStockBase
    {
        Systems GetSystems();

        Dictionary<int, T> getAllAttached<T>() where T : class, IStockAttachment;

        T getAttachment<T>(int port) where T : class, IStockAttachment;

        bool attachItem(IStockAttachment item, int port);

        IStockAttachment detachItem(int port);

        IStockAttachment ClearPort(int port);

        bool IsClearPort(int port);
    }
}
