using AutoMapper;
using CALRIDEX.PRIRORIO.Core.TypeMapper;

namespace CALRIDEX.PRIVELIX.Application.MapperProfiles
{
    /// <summary>
    /// 類型工廠: AutoMapper mappers over the profiles of this assembly. The configuration is built
    /// and asserted once, when the factory is made.
    /// </summary>
    public class AutoMapperTypeMapperFactory : ITypeMapperFactory
    {
        private readonly MapperConfiguration configuration;

        public AutoMapperTypeMapperFactory()
        {
            configuration = new MapperConfiguration(cfg => cfg.AddProfile(new Profiles()));
            configuration.AssertConfigurationIsValid();
        }

        public ITypeMapper Create()
        {
            return new AutoMapperTypeMapper(configuration.CreateMapper());
        }
    }

    /// <summary>
    /// 類型轉換 through an AutoMapper mapper.
    /// </summary>
    public class AutoMapperTypeMapper : ITypeMapper
    {
        private readonly IMapper mapper;

        public AutoMapperTypeMapper(IMapper mapper)
        {
            this.mapper = mapper;
        }

        public TTarget Map<TSource, TTarget>(TSource source)
            where TSource : class
            where TTarget : class, new()
        {
            return mapper.Map<TSource, TTarget>(source);
        }

        public TTarget Map<TTarget>(object source) where TTarget : class, new()
        {
            return mapper.Map<TTarget>(source);
        }
    }
}
