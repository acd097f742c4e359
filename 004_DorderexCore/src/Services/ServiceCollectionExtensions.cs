/*
 * Registers the billing gate with a scoped lifetime, giving one BillingGate instance per scope,
 * and returns the collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Core.Services
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddDorderexBilling(this IServiceCollection services)
        {
            services.AddScoped<IBillingGate, BillingGate>();
            return services;
        }
    }
}
