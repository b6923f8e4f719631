// Stand-in for the MelveMex PC program's side of the app exchange: pairs with the app through the relay,
// then answers each transfer with the PcTransferData of a JSON file and prints the AppTransferData it received.
// Usage: SyncClient CUSTOMER_ID PAIRING_CODE [RELAY_URL] [PC_DATA_JSON]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveMex.Sync.AppData;
using MelveMex.Sync.Client.Services;
using Newtonsoft.Json;

public static class Program
{
    private class UrlListService : IUrlListService
    {
        public string UrlList { get; set; }
    }

    public static async Task Main(string[] args)
    {
        // Customer ID and pairing code (args[1]) are required, and a missing one throws
        // IndexOutOfRangeException.
        var customerId = args[0];
        var relay = args.Length > 2 ? args[2] : "http://127.0.0.1:5080/appsync";
        var pcData = File.ReadAllText(args.Length > 3 ? args[3] : Path.Combine(AppContext.BaseDirectory, "pcdata.json"));
        // The list handed to HttpConnectionsService names the relay as its only host, with no URLs
        // and a UTC timestamp in yyyyMMddHHmmss form.
        var urlList = new UrlListService
        {
            UrlList = JsonConvert.SerializeObject(new { timestamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss"), urls = new string[0], hosts = new[] { relay } })
        };
        var crypto = new CryptoService();
        var connections = new HttpConnectionsService(urlList);
        using var cancel = new CancellationTokenSource();
        // Setting e.Cancel keeps the process alive on Ctrl+C, so the token can end a pending
        // pairing or transfer and the loop stops at its next check.
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; cancel.Cancel(); };

        Console.WriteLine($"PC wartet auf die App (Kunde {customerId}, Code {args[1]}) über {relay} ...");
        // Besides sending the customer name to the app, the callback prints what the app reports
        // during pairing.
        var pairing = await new PcPairingService(crypto, connections).PairAsync(customerId, args[1],
            new Dictionary<string, object> { { "customerName", "Hebammenpraxis Leipzig" } },
            data =>
            {
                Console.WriteLine("App meldet: " + JsonConvert.SerializeObject(data));
                return Task.CompletedTask;
            }, cancel.Token);
        Console.WriteLine($"Gekoppelt mit {pairing.DeviceModel} ({pairing.DevicePlatform}, {pairing.DeviceUuid}), Transferverbindung {pairing.TransferConnectionId}");

        // Each pass runs one transfer on the paired connection with the same keys, so one pairing
        // serves every transfer until cancellation.
        while (!cancel.IsCancellationRequested)
        {
            await new PcTransferService(crypto, connections).TransferAsync(customerId, pairing.TransferConnectionId,
                pairing.AppPublicKey, pairing.PcPrivateKey, (data, token) =>
                {
                    // The app's bytes are read as UTF-8 JSON of AppTransferData. The reply is the
                    // file text read once at start, so every transfer answers with the same
                    // PcTransferData.
                    var appData = JsonConvert.DeserializeObject<AppTransferData>(Encoding.UTF8.GetString(data));
                    Console.WriteLine("Von der App erhalten:");
                    Console.WriteLine(JsonConvert.SerializeObject(appData, Formatting.Indented));
                    return Task.FromResult(Encoding.UTF8.GetBytes(pcData));
                }, cancel.Token);
            Console.WriteLine("Übertragung abgeschlossen.");
        }
    }
}
