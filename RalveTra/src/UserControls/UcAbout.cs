using RalveTra.UseCase;

namespace RalveTra.UserControls
{
    /// <summary>
    /// The product, its version, maker, copyright and to whom it is authorised.
    /// </summary>
    public class UcAbout : UcBase
    {
        public UcAbout() : this(SettingsManager.Resolve().Product)
        {
        }

        internal UcAbout(ProductInfo product)
        {
            Name = Page.UcAbout.ToString();
            var column = PageLayout.Column(dbpanel_Base, product.Title);
            foreach (var line in new[] { "Version " + product.Version, product.CompanyName, product.Copyright, "Authorised to " + product.AuthorizedName + " " + product.AuthorizedDescription })
                column.Controls.Add(PageLayout.Text(line));
        }
    }
}
