// Stand-in for the tourism content API (a server that can't be had here): it answers the routes
// that ApiService calls, computed from data.json and the request.
QuaroVio.ContentApi.ContentApiServer.Create(args.Length > 0 ? args[0] : QuaroVio.ContentApi.ContentApiServer.DefaultUrl).Run();
