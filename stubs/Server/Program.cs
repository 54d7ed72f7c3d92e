// Stand-in for the app's backend web API (api, cdn and payroll hosts); see ServerApp.
var app = Server.ServerApp.Create(args);
app.Run();
