using AutoMapper;
using CALRIDEX.PRIVELIX.Application.Entity.Customer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CALRIDEX.PRIRORIO.Common.Extensions;
using System.Data;
using CALRIDEX.PRIVELIX.Application.Entity.Statistics;
using System.Data.Common;
using CALRIDEX.PRIRORIO.Core.Utils;
using CALRIDEX.PRIVELIX.Application.Entity;


namespace CALRIDEX.PRIVELIX.Application.MapperProfiles
{
    /// <summary>
    /// AutoMapper profile. Its rules take effect only once the profile is added to the mapper
    /// configuration.
    /// </summary>
    internal class Profiles : Profile
    {
        protected override void Configure()
        {
            // Copies each public property declared on CustomerInfo itself into a Hashtable keyed
            // by property name. Inherited properties are not copied because of DeclaredOnly.
            Mapper.CreateMap<CustomerInfo, IDictionary>()
                .Include<CustomerInfo, Hashtable>()//由于AutoMapper默认不支持映射Hashtable，只能通过此方式映射
                .ConstructUsing((context) =>
                {
                    var ht = new Hashtable();
                    context.SourceType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public).Each(p =>
                    {
                        // The value is read by reflection and stored as is. A null property gives
                        // a null entry, not a missing key.
                        ht.Add(p.Name, p.GetValue(context.SourceValue, null));
                    });
                    return ht;
                });
            // Throws when the profile loads if any mapping is incomplete, so the fault shows at
            // startup rather than at the first map call.
            Mapper.AssertConfigurationIsValid();
        }
    }

    public class StringIntConverter : ITypeConverter<object, int?>
    {
        /// <summary>
        /// Null, empty or whitespace input maps to null. Any other text must parse, or int.Parse
        /// throws.
        /// </summary>
        public int? Convert(ResolutionContext context)
        {
            if (context.SourceValue == null || string.IsNullOrWhiteSpace(context.SourceValue.ToString()))
                return null;
            return int.Parse(context.SourceValue.ToString());
        }
    }

    public class StringDateTimeConverter : ITypeConverter<object, DateTime?>
    {
        /// <summary>
        /// Uses DateTime.Parse with the current culture, so the accepted date formats depend on the
        /// machine's settings.
        /// </summary>
        public DateTime? Convert(ResolutionContext context)
        {
            if (context.SourceValue == null || string.IsNullOrWhiteSpace(context.SourceValue.ToString()))
                return null;
            return DateTime.Parse(context.SourceValue.ToString());
        }
    }

    public class StringDecimalConverter : ITypeConverter<object, decimal?>
    {
        /// <summary>
        /// Uses decimal.Parse with the current culture, so the decimal separator depends on the
        /// machine's settings.
        /// </summary>
        public decimal? Convert(ResolutionContext context)
        {
            if (context.SourceValue == null || string.IsNullOrWhiteSpace(context.SourceValue.ToString()))
                return null;
            return decimal.Parse(context.SourceValue.ToString());
        }
    }

    internal static class MapperExtension
    {
        public static void ReadAsInt(this IMemberConfigurationExpression<IDataReader> memberConfigExp, string fieldName)
        {
            // These helpers map a reader column by name. A missing column fails at map time, not
            // when the mapping is configured.
            memberConfigExp.MapFrom(r => r.GetNullableInt(fieldName));
        }
        public static void ReadAsDecimal(this IMemberConfigurationExpression<IDataReader> memberConfigExp, string fieldName)
        {
            memberConfigExp.MapFrom(r => r.GetNullableDecimal(fieldName));
        }
        public static void ReadAsDateTime(this IMemberConfigurationExpression<IDataReader> memberConfigExp, string fieldName)
        {
            memberConfigExp.MapFrom(r => r.GetNullableDateTime(fieldName));
        }
        public static void Read(this IMemberConfigurationExpression<IDataReader> memberConfigExp, string fieldName)
        {
            memberConfigExp.MapFrom(r => r[fieldName]);
        }
    }
}
