/*
 * Contract that takes a version string and asynchronously returns an InfoVersion.
 */
using System;
using System.Threading.Tasks;
using DordeNex.Class;

namespace DordeNex.Repo
{
    public interface Iversionrepo
    {
        Task<InfoVersion> Getversion(string Version);
    }
}
