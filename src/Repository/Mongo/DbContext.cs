/*
 * Opens a MongoDB client from configuration and exposes the payments collection. Outside the
 * Development environment the client authenticates with the configured user, password and database
 * name. In Development it connects without credentials. Startup registers it per scope, so each
 * request scope builds its own client.
 */
using EvmeTo.Repository.Mongo.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using MongoDB.Driver;

namespace EvmeTo.Repository.Mongo
{
    public class DbContext
    {
        public IMongoCollection<Payment> Payments { get; set; }

        public DbContext(IConfiguration configuration, IHostEnvironment env)
        {
            string databaseName = configuration["DatabaseSettings:Mongo:DatabaseName"];
            string userName = configuration["DatabaseSettings:Mongo:Username"];
            string userPassword = configuration["DatabaseSettings:Mongo:Password"];
            string mongoServerUrl = configuration["DatabaseSettings:Mongo:ServerUrl"];

            MongoClientSettings settings;
            if (!env.IsDevelopment())
            {
                // The database name also serves as the credential's authentication source.
                MongoCredential credential = MongoCredential.CreateCredential(databaseName, userName, userPassword);
                settings = new MongoClientSettings
                {
                    Credential = credential,
                    Server = new MongoServerAddress(mongoServerUrl)
                };
            }
            else
            {
                settings = new MongoClientSettings
                {
                    Server = new MongoServerAddress(mongoServerUrl)
                };
            }

            var client = new MongoClient(settings);
            var database = client.GetDatabase(databaseName);
            // The collection name comes from its own configuration key, separate from the database
            // name.
            Payments = database.GetCollection<Payment>(configuration["DatabaseSettings:Mongo:CollectionName"]);
        }
    }
}
