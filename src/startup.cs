using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;

namespace DORROLOR
{
    public class startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddCors(o => o.AddPolicy("DORROLOR", p => p.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader()));
            services.AddControllers();
        }

        public void Configure(IApplicationBuilder app)
        {
            // The controllers read the request body synchronously (StreamReader.ReadToEnd), which
            // the server refuses unless it is allowed, on Kestrel as on any other server.
            app.Use((context, next) =>
            {
                context.Features.Get<IHttpBodyControlFeature>().AllowSynchronousIO = true;
                return next();
            });
            app.UseRouting();
            app.UseCors();
            app.UseEndpoints(e => e.MapControllers());
        }
    }
}
