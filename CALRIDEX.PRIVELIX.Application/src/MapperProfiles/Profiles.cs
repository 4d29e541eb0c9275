/*
 * AutoMapper configuration. One profile maps CustomerInfo to a Hashtable keyed by property name.
 * Three type converters turn any object's ToString text into a nullable int, DateTime or decimal,
 * with blank input giving null. Extension methods let IDataReader member mappings read a named
 * column, either through the GetNullable* reader helpers or raw.
 */
using AutoMapper;
using CALRIDEX.PRIVELIX.Application.Entity.Customer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CALRIDEX.PRIRORIO.Common.Extensions;
using System.Data;
using System.Data.Common;
using CALRIDEX.PRIRORIO.Core.Utils;
using CALRIDEX.PRIVELIX.Application.Entity;


namespace CALRIDEX.PRIVELIX.Application.MapperProfiles
{
    internal class Profiles : Profile
    {
        public Profiles()
        {
            // MemberList.None turns off destination-member validation. ConstructUsing builds the
            // whole result, so no per-member mapping happens.
            CreateMap<CustomerInfo, Hashtable>(MemberList.None)//由于AutoMapper默认不支持映射Hashtable，只能通过此方式映射
                .ConstructUsing((src, context) =>
                {
                    var ht = new Hashtable();
                    // DeclaredOnly limits the copy to properties declared on the source's runtime
                    // type, leaving inherited ones out. Null property values are stored as null
                    // entries.
                    src.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public).Each(p =>
                    {
                        ht.Add(p.Name, p.GetValue(src, null));
                    });
                    return ht;
                });
            // The mapper factory asserts the configuration when it loads this profile, so an
            // incomplete mapping shows at startup rather than at the first map call.
        }
    }

    public class StringIntConverter : ITypeConverter<object, int?>
    {
        public int? Convert(object source, int? destination, ResolutionContext context)
        {
            // Null, empty or whitespace input gives null rather than an exception.
            if (source == null || string.IsNullOrWhiteSpace(source.ToString()))
                return null;
            // int.Parse uses the current culture and tolerates surrounding spaces: " 12 " gives
            // 12, while "12.5" or "abc" throw FormatException.
            return int.Parse(source.ToString());
        }
    }

    public class StringDateTimeConverter : ITypeConverter<object, DateTime?>
    {
        public DateTime? Convert(object source, DateTime? destination, ResolutionContext context)
        {
            if (source == null || string.IsNullOrWhiteSpace(source.ToString()))
                return null;
            // DateTime.Parse reads the text in the current culture, so the same string can parse
            // differently, or fail, on machines with other regional settings.
            return DateTime.Parse(source.ToString());
        }
    }

    public class StringDecimalConverter : ITypeConverter<object, decimal?>
    {
        public decimal? Convert(object source, decimal? destination, ResolutionContext context)
        {
            if (source == null || string.IsNullOrWhiteSpace(source.ToString()))
                return null;
            // decimal.Parse uses the current culture's separators, so "1,5" and "1.5" are read
            // differently depending on the machine.
            return decimal.Parse(source.ToString());
        }
    }

    internal static class MapperExtension
    {
        public static void ReadAsInt<TDestination, TMember>(this IMemberConfigurationExpression<IDataReader, TDestination, TMember> memberConfigExp, string fieldName)
        {
            memberConfigExp.MapFrom(r => r.GetNullableInt(fieldName));
        }
        public static void ReadAsDecimal<TDestination, TMember>(this IMemberConfigurationExpression<IDataReader, TDestination, TMember> memberConfigExp, string fieldName)
        {
            memberConfigExp.MapFrom(r => r.GetNullableDecimal(fieldName));
        }
        public static void ReadAsDateTime<TDestination, TMember>(this IMemberConfigurationExpression<IDataReader, TDestination, TMember> memberConfigExp, string fieldName)
        {
            memberConfigExp.MapFrom(r => r.GetNullableDateTime(fieldName));
        }
        public static void Read<TDestination, TMember>(this IMemberConfigurationExpression<IDataReader, TDestination, TMember> memberConfigExp, string fieldName)
        {
            // The indexer returns the raw column value, so a database null arrives as DBNull.Value
            // instead of null, unlike the ReadAs* variants.
            memberConfigExp.MapFrom(r => r[fieldName]);
        }
    }
}
