namespace RalveTra.UseCase
{
    /// <summary>
    /// Holds the product's names and texts. Each value is set once, in the constructor.
    /// </summary>
    public class ProductInfo
    {
        public ProductInfo(string name, string version, string authorizedName, string authorizedDescription, string title, string companyName, string copyright)
        {
            Name = name;
            Version = version;
            AuthorizedName = authorizedName;
            AuthorizedDescription = authorizedDescription;
            Title = title;
            CompanyName = companyName;
            Copyright = copyright;
        }

        public string Name { get; }
        public string Version { get; }
        public string AuthorizedName { get; }
        public string AuthorizedDescription { get; }
        public string Title { get; }
        public string CompanyName { get; }
        public string Copyright { get; }
    }

    /// <summary>
    /// These two interfaces only name the generic use case with their own input and output types.
    /// </summary>
    public interface LaunchUseCase : DDD.UseCase<LaunchInput, LaunchOutput>
    {
    }

    public interface VersionUpdateUseCase : DDD.UseCase<VersionUpdateInput, VersionUpdateOutput>
    {
    }
}
