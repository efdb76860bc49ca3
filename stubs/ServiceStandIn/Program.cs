// Stand-in for the broker and the other HTTP services the client calls (see the README).
var app = WebApplication.CreateBuilder(args).Build();
app.MapGet("/ping", () => "healthy");
app.Run();
