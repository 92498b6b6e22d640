// Stand-in for the ISP's back end: MyDalteniaRest.svc and AppRest.svc, with the chat server beside them.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
Store.Load(app.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
Rest.Map(app, "/MyDalteniaRest.svc");
Rest.Map(app, "/AppRest.svc");
Rest.MapFiles(app);
Rest.MapDebug(app);
ChatServer.Map(app);
app.Run();
