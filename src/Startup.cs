/*
 * Registers controllers and, as scoped, the payment service, repository and Mongo context, then
 * builds the HTTP pipeline. Middleware runs in the order added, so earlier entries wrap the later
 * ones.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using EvmeTo.Repository.Mongo;
using EvmeTo.Repository.Mongo.Interfaces;
using EvmeTo.Services;
using EvmeTo.Services.Interfaces;
using EvmeTo.Middleware;

namespace EvmeTo
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();

            services.AddScoped<IPaymentService, PaymentService>();
            services.AddScoped<IPaymentRepository, PaymentRepository>();
            services.AddScoped<DbContext>();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Placed ahead of logging, routing and endpoints so it sees the exceptions they throw.
            // In Development the developer page still wraps it.
            app.UseCustomExceptionHandler();

            app.UseMiddleware<HttpLogMiddleware>();

            app.UseHttpsRedirection();

            app.UseRouting();

            // Must sit between routing and endpoints so it can see the selected endpoint.
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
