/*
 * Builds the Json.NET settings used to write and read game data, each with the same converters for
 * enums, ISO dates, int/string tuples and TimeSpan. The Create methods return a new settings
 * object on each call, so a caller can add converters to it without affecting anyone else.
 * WriterSettings and ReaderSettings instead build one instance lazily and return that same shared
 * object every time, guarded by a single lock.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization.Formatters;
using Match3;

namespace GameServer
{
    public static class SerializerSettings
    {
        // JsonSerializer isn't thread safe so lock when creating.
        static readonly object padlock = new object();

        /// <summary>
        /// Cached shared instances, null until the first read of WriterSettings or ReaderSettings
        /// and never replaced after that.
        /// </summary>
        static JsonSerializerSettings _serializerSettings;
        static JsonSerializerSettings _deserializerSettings;

        /// <summary>
        /// By default, type names are written only where the runtime type differs from the declared
        /// type, with full assembly names, and nulls and members equal to their default value are
        /// left out.
        /// </summary>
        public static JsonSerializerSettings CreateWriterInstance(
            TypeNameHandling typeNameHandling = TypeNameHandling.Auto,
            FormatterAssemblyStyle typeNameAssemblyFormat = FormatterAssemblyStyle.Full,
            NullValueHandling nullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling defaultValueHandling = DefaultValueHandling.Ignore)
        {
            var instance = new JsonSerializerSettings
            {            
                TypeNameHandling = typeNameHandling,
                TypeNameAssemblyFormat = typeNameAssemblyFormat,
                NullValueHandling = nullValueHandling,
                DefaultValueHandling = defaultValueHandling
            };
            // Writes enum values by name rather than by number.
            instance.Converters.Add(new StringEnumConverter());
            instance.Converters.Add(new IsoDateTimeConverter());
            instance.Converters.Add(new TupleConverter<int, int>());
            instance.Converters.Add(new TupleConverter<int, string>());
            instance.Converters.Add(new TupleConverter<string, int>());
            instance.Converters.Add(new TimeSpanConverter());

            return instance;
        }

        public static JsonSerializerSettings WriterSettings
        {
            get
            {
                // The unlocked check skips the lock once the instance exists; the check inside the
                // lock stops two threads that both saw null from each building an instance.
                if (_serializerSettings == null)
                {
                    lock (padlock)
                    {
                        if (_serializerSettings == null)
                        {
                            _serializerSettings = CreateWriterInstance();
                        }
                    }
                }

                return _serializerSettings;
            }
        }

        public static JsonSerializerSettings CreateReaderInstance()
        {
            // Populate gives members missing from the JSON their default value, which matches the
            // writer leaving those members out.
            var instance = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                DefaultValueHandling = DefaultValueHandling.Populate,
                NullValueHandling = NullValueHandling.Ignore
            };
            instance.Converters.Add(new StringEnumConverter());
            instance.Converters.Add(new IsoDateTimeConverter());
            instance.Converters.Add(new TupleConverter<int, int>());
            instance.Converters.Add(new TupleConverter<int, string>());
            instance.Converters.Add(new TupleConverter<string, int>());
            instance.Converters.Add(new TimeSpanConverter());

            return instance;
        }

        public static JsonSerializerSettings ReaderSettings
        {
            get
            {
                if (_deserializerSettings == null)
                {
                    lock (padlock)
                    {
                        if (_deserializerSettings == null)
                        {
                            _deserializerSettings = CreateReaderInstance();
                        }
                    }
                }

                return _deserializerSettings;
            }
        }
    }
}
