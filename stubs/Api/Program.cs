// Runs the stand-in of the app's web API alone: dotnet run --project stubs/Api [-- URL]
var (app, url) = await Api.ApiServer.StartAsync(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
Console.WriteLine("API stand-in listening on " + url);
await app.WaitForShutdownAsync();
