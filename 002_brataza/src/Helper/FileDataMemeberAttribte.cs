/*
 * Custom attribute whose only data is a settable Name string.
 */
using System;

namespace brataza.Helper
{
    class FileDataMemeberAttribte:Attribute
    {
        public string Name { get; set; }
    }
}
