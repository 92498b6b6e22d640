// Stand-in for the ISP's back end: MyDalteniaRest.svc and AppRest.svc, with the chat server beside them.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
// Repeated slashes count as one, as the real host takes them: the app sends "//F" when it runs a request again.
app.Use((c, next) => { c.Request.Path = System.Text.RegularExpressions.Regex.Replace(c.Request.Path.Value ?? "", "/{2,}", "/"); return next(); });
app.UseRouting();
Store.Load(app.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
Rest.Map(app, "/MyDalteniaRest.svc");
Rest.Map(app, "/AppRest.svc");
Rest.MapFiles(app);
Rest.MapDebug(app);
ChatServer.Map(app);
app.Run();
