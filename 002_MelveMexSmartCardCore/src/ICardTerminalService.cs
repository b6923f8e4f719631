/*
 * Creates terminals from an options dictionary, which defaults to null, and lists the allowed
 * values for one option key.
 */
using MelveMex.SmartCard.Core.Commands;
using MelveMex.SmartCard.Core.Data;
using System.Collections.Generic;

namespace MelveMex.SmartCard.Core
{
    public interface ICardTerminalService
    {
        IEnumerable<object> GetSupportedOptionValues(string key);

        ICardTerminal GetCardTerminal(IDictionary<string, object> options = null);
    }
}
