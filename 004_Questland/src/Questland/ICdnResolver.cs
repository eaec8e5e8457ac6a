/*
 * Contract for resolving, setting up and reading a CDN address string, including whether
 * resolution has happened.
 */
namespace Questland
{
    public interface ICdnResolver
    {
        bool IsCdnResolved { get; }

        void ResolveCdn();

        string GetCdn();

        void Setup( string cdn );
    }
}
